/*
 * Presents a float stored across two 16-bit registers. Assigning FloatValue encodes it with
 * FloatWireCodec in CurrentEndianness, writes the two words into Register1 and Register2,
 * refreshes the hex byte string, and raises FloatValueChangedEvent before PropertyChanged.
 * Byte-order changes come in through the embedded endiannessDataHolder, whose event updates
 * CurrentEndianness and then either refreshes the bytes or re-encodes the registers. The
 * constructor seeds the value by decoding the registers' current words.
 */
using Serial_Wizard.UserControls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using ByteOrder = Serial_Wizard.DataClasses.EndiannnessDataHolder.ByteOrder;

namespace Serial_Wizard.DataClasses
{
    public class FloatDataHolder : INotifyPropertyChanged
    {
        public UshortRegisterDataHolder Register1 { get; set; }
        public UshortRegisterDataHolder Register2 { get; set; }

        private ByteOrder currentEndianness;
        public ByteOrder CurrentEndianness { get => currentEndianness; set {
                currentEndianness = value;
                Notify();
            } }

        //UI
        public string FullRegisterAdressText { get; set; }
        public string FullRegisterNumberText { get; set; }
        
        private string floatBytesView = "";
        public string FloatBytesView { get => floatBytesView; set 
            { 
                floatBytesView = value;
                Notify(); 
            }
        }

        private float floatValue;
        public float FloatValue { get { return floatValue; } 
                                  set {
                                        floatValue = value;

                                        var words = FloatWireCodec.Encode(value, CurrentEndianness);
                                        if (Register1 != null)
                                            Register1.RegisterValue = words.Item1;
                                        if (Register2 != null)
                                            Register2.RegisterValue = words.Item2;
                                        UpdateBytes();
                                        FloatValueChangedEvent?.Invoke(this, value);
                                        Notify();
                                      } }

        public EndiannnessDataHolder endiannessDataHolder = new EndiannnessDataHolder();

        public event PropertyChangedEventHandler? PropertyChanged;
        public delegate void FloatValueChangedEventHandler(object sender, float value);
        public event FloatValueChangedEventHandler? FloatValueChangedEvent;

        private void Notify([CallerMemberName] string name = "")
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Register1 and Register2 must be assigned before FloatValue below, because its setter
        /// writes into them; item1 and item2 are read only later, inside the endianness handler.
        /// </summary>
        public FloatDataHolder(UshortRegisterDataHolder register1, UshortRegisterDataHolder register2,
                                        HoldingRegisterItemView item1, HoldingRegisterItemView item2,  ByteOrder order = ByteOrder.BigEndian)
        {
            this.Register1 = register1;
            this.Register2 = register2;

            CurrentEndianness = order;
            // Set before subscribing, so this first assignment does not run the handler.
            endiannessDataHolder.ByteOrderEnum = order;
            endiannessDataHolder.EndiannessChangedEvent += (_, byteOrder) =>
            {
                CurrentEndianness = byteOrder;
                // When either item is a slave window, only the byte display changes and the
                // register words stay as they are.
                if (item1.isSlaveWindow || item2.isSlaveWindow)
                    UpdateBytes();
                else
                    FloatValue = floatValue;            // re-encode the number in the new byte order
            };

            // With addresses 16 and 17 this gives "0x0010 / 0011": only the first address carries
            // the 0x prefix.
            FullRegisterAdressText = $"0x{register1.DataAddress:X4} / {register2.DataAddress:X4}";
            FullRegisterNumberText = $"{register1.RegisterNumber:D4} / {register2.RegisterNumber:D4}";

            // The casts keep the value because RegisterValue is held in 0..65535; the decoded
            // number is then encoded back into the same registers by the FloatValue setter.
            FloatValue = FloatWireCodec.Decode((ushort)register1.RegisterValue, (ushort)register2.RegisterValue, order);
        }

        private void UpdateBytes()
        {
            (ushort word1, ushort word2) = FloatWireCodec.Encode(floatValue, CurrentEndianness);
            // Splits each word into its high and low byte, so words 0x4049 and 0x0FDB show as "40
            // 49 0F DB"; it encodes the floatValue field, which the FloatValue setter updates
            // first.
            FloatBytesView = $"{word1 >> 8:X2} {word1 & 0xFF:X2} {word2 >> 8:X2} {word2 & 0xFF:X2}";
        }

    }
}
