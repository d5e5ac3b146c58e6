/*
 * Holds one 16-bit register's number, address and value for data binding, plus a flag marking the
 * register as part of a float. RegisterNumber, DataAddress and RegisterValue notify through
 * PropertyChanged, while IsFloat reports only through IsFloatValueChangedEvent.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Serial_Wizard.DataClasses
{

    public class UshortRegisterDataHolder : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler? PropertyChanged;
        public delegate void IsFloatValueChangedEventHandler(object sender, bool Isfloat);
        public event IsFloatValueChangedEventHandler? IsFloatValueChangedEvent;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool isFloat = false;
        public bool IsFloat { get { return isFloat; } set
            {
                 this.isFloat = value;
                 // Raised on every assignment, even when the flag does not change, and no
                 // PropertyChanged is raised for IsFloat.
                 IsFloatValueChangedEvent?.Invoke(this, isFloat);
            } }

        //UI
        private int registerNumber;
        public int RegisterNumber { get { return registerNumber; } set
            {
                this.registerNumber = value;
                NotifyPropertyChanged();
            }}

        private int dataAddress;
        public int DataAddress { get { return dataAddress; } 
                                 set {
                                        this.dataAddress = value;
                                        NotifyPropertyChanged();
                                     }
        }

        private int registerValue;
        public int RegisterValue { get { return registerValue; } 
                                   set {
                                         // Values outside 0..65535 throw, so 70000 or -1 leaves
                                         // the stored value untouched; this range also lets
                                         // callers cast the value to ushort without loss.
                                         if (value < 0 || value > 65535)
                                            throw new ArgumentOutOfRangeException(nameof(value), "Register values must be between 0 and 65535.");
                                         // Assigning the current value returns here without
                                         // notifying, so writing 0x1234 twice raises
                                         // PropertyChanged once.
                                         if (this.registerValue == value)
                                            return;
                                         this.registerValue = value;
                                         NotifyPropertyChanged();
                                       }
        }
    }
}
