/*
 * Builds Modbus RTU write-single-register requests (function 0x06) from a slave address, a
 * register address and a 16-bit value entered in this window. Each request then goes either onto
 * the shared ModbusRTUMaster message queue or into the AutoSendManager collection. The view model
 * holds the bound register address and value, but the slave byte in the frame is parsed from the
 * combo box text. Preview handlers filter typed text so a decimal or hex field can only hold a
 * number no larger than 65535. Closing only hides the window, so one instance and its state are
 * reused.
 */
using Serial_Wizard.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for WriteSingleAnalogOutputHoldingRegister.xaml
    /// </summary>
    public partial class WriteSingleAnalogOutputHoldingRegister : Window
    {
        /// <summary>
        /// Set as DataContext in the constructor; both frame builders read RegisterAddress and
        /// ValueDecimal from it.
        /// </summary>
        private WriteSingleAnalogOutputHoldingRegisterViewModel writeSingleAnalogOutputHoldingRegisterViewModel = new WriteSingleAnalogOutputHoldingRegisterViewModel();
        private ModbusRTUMaster modbusRTUMasterInstancence = ModbusRTUMaster.GetInstance();
        public WriteSingleAnalogOutputHoldingRegister()
        {
            InitializeComponent();
            RequestFields.Configure(this);
            this.DataContext = writeSingleAnalogOutputHoldingRegisterViewModel;
            PopulateSlaveAddressComboBox();
            // The status handler is attached only if the master view already exists when this
            // window is built; otherwise sendButton keeps the enabled state the XAML gives it.
            if(ModbusRTUMasterView.modbusRTUMasterViewInstance != null)
            {
                ModbusRTUMasterView.modbusRTUMasterViewInstance.SerialConnectionStatusChanged += ModbusRTUMasterViewInstance_SerialConnectionStatusChanged;
            }
        }

        /// <summary>
        /// Only Send follows the connection state; the add-to-queue button is not touched, so
        /// frames can still be stored for auto-send while disconnected.
        /// </summary>
        private void ModbusRTUMasterViewInstance_SerialConnectionStatusChanged(bool isConnected)
        {
            sendButton.IsEnabled = isConnected;
        }

        /// <summary>
        /// Adds slave addresses 1 to 247 as zero-padded text, e.g. 7 becomes "007", so item index i
        /// stands for address i + 1.
        /// </summary>
        private void PopulateSlaveAddressComboBox()
        {
            for(int i = 1; i <= 247; i++)
            {
                slaveAddressComboBox.Items.Add(i.ToString().PadLeft(3, '0'));
            }
            slaveAddressComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Cancelling the close and hiding keeps this instance, its entered values and its event
        /// subscription alive for the next time it is shown.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private bool IsMatch(String input)
        {
            return Regex.IsMatch(input, @"^[0-9]*$");
        }

        private bool IsMatchHex(String input)
        {
            return Regex.IsMatch(input, @"^[0-9A-Fa-f]*$");
        }

        /// <summary>
        /// Rebuilds the text the box would hold once the typed text replaces the current selection,
        /// and refuses it if that is not an int or exceeds 65535; e.g. with "6553" and the caret at
        /// the end, typing "6" gives 65536 and is refused. The last check on the typed text alone
        /// refuses a sign such as "+", which int.TryParse would accept.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox is null) return;
            int value;
            if (int.TryParse(textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text), out value))
            {
                if (value > 65535)
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                e.Handled = true;
                return;
            }
            e.Handled = !IsMatch(e.Text);
        }

        /// <summary>
        /// Parses the would-be text as hexadecimal; an empty result is refused, more than eight
        /// digits overflow into the catch, and eight digits with the top bit set parse as a
        /// negative int. The range check then refuses anything outside 0 to 65535, so "FFFF"
        /// (65535) passes but "10000" (65536) does not.
        /// </summary>
        private void hexTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox is null) return;
            var resultingString = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
            if(resultingString.Length == 0)
            {
                e.Handled = true;
                return;
            }
            int value = 0;
            bool success = true;
            try
            {
                success = int.TryParse(int.Parse(resultingString, System.Globalization.NumberStyles.HexNumber).ToString(), out value);
            }
            catch (Exception)
            {
                success = false;
            }
            if (success)
            {
                if (value is < 0 or > 65535)
                {
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                e.Handled = true;
                return;
            }
            e.Handled = !IsMatchHex(e.Text);
        }

        /// <summary>
        /// Swallows the Space key before the text box handles it, so spaces are kept out apart from
        /// the text-input filter.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox) return;
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void hexTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox) return;
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Index 0 is address 1, matching the fill order.
        /// </summary>
        private void slaveAddressComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            writeSingleAnalogOutputHoldingRegisterViewModel.SlaveAdress = (byte)(slaveAddressComboBox.SelectedIndex + 1);
        }

        /// <summary>
        /// Sends one frame at once; it stops without sending if either ConfigurationRange check
        /// returns false or the value lies outside 0 to 65535.
        /// </summary>
        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            if(!ConfigurationRange.Commit(this))
            {
                return;
            }
            if(!ConfigurationRange.Request(this, writeSingleAnalogOutputHoldingRegisterViewModel.RegisterAddress, 1, 1))
            {
                return;
            }

            int registerValue = writeSingleAnalogOutputHoldingRegisterViewModel.ValueDecimal;
            if(registerValue < 0 || registerValue > 65535)
            {
                WorkspaceMessageBox.Show(this, "Use a register value from 0 to 65535.", "Request value", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            // Layout: slave, 0x06, address high then low, value high then low, then a CRC over
            // those six bytes. For slave 1, register 0x0010 and value 255 the bytes are 01 06 00
            // 10 00 FF plus two CRC bytes, eight in all.
            List<byte> sendBuffer = new List<byte>();
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(writeSingleAnalogOutputHoldingRegisterViewModel.RegisterAddress);
            ushort registerVal = (ushort)writeSingleAnalogOutputHoldingRegisterViewModel.ValueDecimal;
            sendBuffer.Add(slaveAddress); //Modbus slave address
            sendBuffer.Add(0x06); //Function
            // BitConverter uses the machine's byte order, low byte first on little-endian hosts;
            // Reverse then puts the high byte first, so 0x1234 goes out as 12 34.
            sendBuffer.AddRange(BitConverter.GetBytes(startAddress).Reverse()); //Starting Address
            sendBuffer.AddRange(BitConverter.GetBytes(registerVal).Reverse()); //Register value
            ushort crc = Utils.CalculateModbusRTUCRC(sendBuffer.ToArray());
            // Unlike the fields before it, the CRC is not reversed, so on a little-endian host its
            // low byte comes first.
            sendBuffer.AddRange(BitConverter.GetBytes(crc)); //CRC 16

            // The queue is shared with the master, so it is only touched while holding the mutex;
            // if the mutex is not acquired within 1000 ms, the frame is dropped with no message.
            if(ModbusRTUMaster.mut.WaitOne(1000))
            {
                modbusRTUMasterInstancence.messageQueue.Enqueue(sendBuffer.ToArray());
                ModbusRTUMaster.mut.ReleaseMutex();
            }
        }

        /// <summary>
        /// Runs the same checks and builds the same 0x06 frame, but stores it in the
        /// AutoSendManager collection with a label and the slave address instead of queueing it.
        /// </summary>
        private void addToQueueButton_Click(object sender, RoutedEventArgs e)
        {
            if(!ConfigurationRange.Commit(this))
            {
                return;
            }
            if(!ConfigurationRange.Request(this, writeSingleAnalogOutputHoldingRegisterViewModel.RegisterAddress, 1, 1))
            {
                return;
            }

            int registerValue = writeSingleAnalogOutputHoldingRegisterViewModel.ValueDecimal;
            if(registerValue < 0 || registerValue > 65535)
            {
                WorkspaceMessageBox.Show(this, "Use a register value from 0 to 65535.", "Request value", MessageBoxButton.OK, MessageBoxImage.None);
                return;
            }

            List<byte> sendBuffer = new List<byte>();
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(writeSingleAnalogOutputHoldingRegisterViewModel.RegisterAddress);
            ushort registerVal = (ushort)writeSingleAnalogOutputHoldingRegisterViewModel.ValueDecimal;
            sendBuffer.Add(slaveAddress); //Modbus slave address
            sendBuffer.Add(0x06); //Function
            sendBuffer.AddRange(BitConverter.GetBytes(startAddress).Reverse()); //Starting Address
            sendBuffer.AddRange(BitConverter.GetBytes(registerVal).Reverse()); //Register value
            ushort crc = Utils.CalculateModbusRTUCRC(sendBuffer.ToArray());
            sendBuffer.AddRange(BitConverter.GetBytes(crc)); //CRC 16

            AutoSendManager.GetInstance().AutosendItemsCollection.Add(new AutosendItemData(sendBuffer.ToArray(), "Write Single Register (06)", slaveAddress));
        }


        /// <summary>
        /// Each setter stores the value and raises PropertyChanged with that property's name so
        /// bound controls refresh.
        /// </summary>
        private class WriteSingleAnalogOutputHoldingRegisterViewModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler? PropertyChanged;
            private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public WriteSingleAnalogOutputHoldingRegisterViewModel()
            {
                // Slave 1 matches the combo box's initial selection at index 0.
                ValueDecimal = 0;
                RegisterAddress = 0;
                SlaveAdress = 1;
            }

            private byte slaveAdress;
            private int registerAddress;
            private int valueDecimal; //The register value, in decimal

            public byte SlaveAdress
            {
                get { return slaveAdress; }
                set { slaveAdress = value; NotifyPropertyChanged(nameof(SlaveAdress)); }
            }

            public int RegisterAddress
            {
                get { return registerAddress; }
                set { registerAddress = value; NotifyPropertyChanged(nameof(RegisterAddress)); }
            }

            public int ValueDecimal
            {
                get { return valueDecimal; }
                set
                {
                    valueDecimal = value;
                    NotifyPropertyChanged(nameof(ValueDecimal));
                }
            }
        }
    }
}
