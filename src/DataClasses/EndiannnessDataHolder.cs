/*
 * Holds the selected byte order and announces each assignment in two ways: PropertyChanged for
 * bindings, and EndiannessChangedEvent carrying the new ByteOrder for code that subscribes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Serial_Wizard.DataClasses
{
    public class EndiannnessDataHolder: INotifyPropertyChanged
    {
        public enum ByteOrder
        {
            BigEndian,
            LittleEndian,
            MixedEndian
        }

        public delegate void EndiannessChangedEventHandler(object sender, ByteOrder byteOrder);
        public event EndiannessChangedEventHandler? EndiannessChangedEvent;

        public event PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ByteOrder byteOrderEnum;
        public ByteOrder ByteOrderEnum {
            get { return byteOrderEnum; }
            set { 
                this.byteOrderEnum = value;
                NotifyPropertyChanged();
                // Raised after PropertyChanged and on every assignment, even when the value is
                // unchanged, so subscribers run their handling again each time.
                EndiannessChangedEvent?.Invoke(this, ByteOrderEnum);
            }
        }
    }
}
