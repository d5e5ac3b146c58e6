/*
 * Builds Modbus RTU write-single-coil requests (function 0x05) from a slave address, a coil
 * address and an on/off state. Each frame is queued on the shared ModbusRTUMaster under its mutex
 * or added to the AutoSendManager collection. Clicking the value control toggles the view model
 * between 0 and 65280 (0xFF00), and the frame carries 0xFF00 for any nonzero value and 0x0000
 * otherwise. The slave byte comes from the combo box text, the coil address field accepts only
 * decimal text up to 65535, and closing only hides the window.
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
    /// Interaction logic for WriteSingleDiscreteOutputCoil.xaml
    /// </summary>
    public partial class WriteSingleDiscreteOutputCoil : Window
    {
        private WriteSingleDiscreteOutputCoilViewModel writeSingleDiscreteOutputCoilViewModel = new WriteSingleDiscreteOutputCoilViewModel();
        private ModbusRTUMaster modbusRTUMasterInstancence = ModbusRTUMaster.GetInstance();

        public WriteSingleDiscreteOutputCoil()
        {
            InitializeComponent();
            RequestFields.Configure(this);
            PopulateSlaveAddressComboBox();
            this.DataContext = writeSingleDiscreteOutputCoilViewModel;
            // The status handler is attached only when the master view already exists at
            // construction time.
            if(ModbusRTUMasterView.modbusRTUMasterViewInstance != null)
            {
                ModbusRTUMasterView.modbusRTUMasterViewInstance.SerialConnectionStatusChanged += ModbusRTUMasterViewInstance_SerialConnectionStatusChanged;
            }
        }

        private void ModbusRTUMasterViewInstance_SerialConnectionStatusChanged(bool isConnected)
        {
            sendButton.IsEnabled = isConnected;
        }

        /// <summary>
        /// Items run "001" to "247", so index i is address i + 1; Convert.ToByte later turns the
        /// selected text, e.g. "017", back into 17.
        /// </summary>
        private void PopulateSlaveAddressComboBox()
        {
            for (int i = 1; i <= 247; i++)
            {
                slaveAddressComboBox.Items.Add(i.ToString().PadLeft(3, '0'));
            }
            slaveAddressComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Hiding instead of closing keeps this instance and its coil state for reuse.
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

        /// <summary>
        /// Flips the coil state: 0 becomes 65280 (0xFF00) and any other value becomes 0; the setter
        /// also updates ValueHex.
        /// </summary>
        private void valueEllipseContentControl_Click(object sender, RoutedEventArgs e)
        {
            writeSingleDiscreteOutputCoilViewModel.ValueDecimal = writeSingleDiscreteOutputCoilViewModel.ValueDecimal == 0 ? 65280 : 0;
        }

        /// <summary>
        /// Sends at once after both ConfigurationRange checks pass; no value check is needed
        /// because the coil field is always 0x0000 or 0xFF00.
        /// </summary>
        private void sendButton_Click(object sender, RoutedEventArgs e)
        {
            if(!ConfigurationRange.Commit(this))
            {
                return;
            }
            if(!ConfigurationRange.Request(this, writeSingleDiscreteOutputCoilViewModel.CoilAddress, 1, 1))
            {
                return;
            }

            // For slave 17 and coil 0x00AC switched on, the bytes before the CRC are 11 05 00 AC
            // FF 00; the two CRC bytes follow, eight bytes in all.
            List<byte> sendBuffer = new List<byte>();
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(writeSingleDiscreteOutputCoilViewModel.CoilAddress);
            ushort coilVal = writeSingleDiscreteOutputCoilViewModel.ValueDecimal == 0 ? (ushort)0 : (ushort)0xFF00;
            sendBuffer.Add(slaveAddress); //Modbus slave address
            sendBuffer.Add(0x05); //Function
            // On a little-endian host, Reverse puts the high byte first for both the address and
            // the coil value.
            sendBuffer.AddRange(BitConverter.GetBytes(startAddress).Reverse()); //Starting Address
            sendBuffer.AddRange(BitConverter.GetBytes(coilVal).Reverse()); //Indication
            ushort crc = Utils.CalculateModbusRTUCRC(sendBuffer.ToArray());
            // The CRC is appended in BitConverter order without Reverse.
            sendBuffer.AddRange(BitConverter.GetBytes(crc)); //CRC 16

            // The queue is only touched while holding the shared mutex; if it is not acquired
            // within 1000 ms, the frame is dropped with no message.
            if(ModbusRTUMaster.mut.WaitOne(1000))
            {
                modbusRTUMasterInstancence.messageQueue.Enqueue(sendBuffer.ToArray());
                ModbusRTUMaster.mut.ReleaseMutex();
            }

        }

        private void coilAdressTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox) return;
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Refuses input unless the text formed by replacing the selection with the typed text
        /// parses as an int no greater than 65535; it also refuses typed text with non-digits, such
        /// as a sign that int.TryParse would allow.
        /// </summary>
        private void coilAdressTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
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

        private bool IsMatch(String input)
        {
            return Regex.IsMatch(input, @"^[0-9]*$");
        }


        /// <summary>
        /// Builds the same 0x05 frame after the same checks, but stores it for auto-send with its
        /// label and slave address instead of queueing it.
        /// </summary>
        private void addToQueueButton_Click(object sender, RoutedEventArgs e)
        {
            if(!ConfigurationRange.Commit(this))
            {
                return;
            }
            if(!ConfigurationRange.Request(this, writeSingleDiscreteOutputCoilViewModel.CoilAddress, 1, 1))
            {
                return;
            }

            List<byte> sendBuffer = new List<byte>();
            byte slaveAddress = Convert.ToByte(slaveAddressComboBox.Text);
            ushort startAddress = Convert.ToUInt16(writeSingleDiscreteOutputCoilViewModel.CoilAddress);
            ushort coilVal = writeSingleDiscreteOutputCoilViewModel.ValueDecimal == 0 ? (ushort)0 : (ushort)0xFF00;
            sendBuffer.Add(slaveAddress); //Modbus slave address
            sendBuffer.Add(0x05); //Function
            sendBuffer.AddRange(BitConverter.GetBytes(startAddress).Reverse()); //Starting Address
            sendBuffer.AddRange(BitConverter.GetBytes(coilVal).Reverse()); //Indication
            ushort crc = Utils.CalculateModbusRTUCRC(sendBuffer.ToArray());
            sendBuffer.AddRange(BitConverter.GetBytes(crc)); //CRC 16

            AutoSendManager.GetInstance().AutosendItemsCollection.Add(new AutosendItemData(sendBuffer.ToArray(), "Write Single Coil (05)", slaveAddress));
        }
    }

    /// <summary>
    /// Holds only the coil address and state, with no slave address, so the frame's slave byte
    /// comes solely from the combo box.
    /// </summary>
    internal class WriteSingleDiscreteOutputCoilViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public WriteSingleDiscreteOutputCoilViewModel()
        {
            ValueDecimal = 0;
            ValueHex = 0;
            CoilAddress = 0;
        }

        private int coilAddress;
        private int valueDecimal;
        private ushort valueHex;


        public int CoilAddress
        {
            get { return coilAddress; }
            set { coilAddress = value; NotifyPropertyChanged(nameof(CoilAddress)); }
        }

        public int ValueDecimal
        {
            get { return valueDecimal; }
            set 
            { 
                valueDecimal = value;
                // Convert.ToUInt16 throws OverflowException for negatives or values over 65535;
                // the only values set here, 0 and 65280, are in range.
                ValueHex = Convert.ToUInt16(value);
                NotifyPropertyChanged(nameof(ValueDecimal));
            }
        }

        public ushort ValueHex
        {
            get { return valueHex; }
            set { valueHex = value; NotifyPropertyChanged(nameof(ValueHex)); }
        }
    }
}
