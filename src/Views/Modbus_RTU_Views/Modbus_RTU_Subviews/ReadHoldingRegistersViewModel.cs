/*
 * Holds the start address and register count that the read-holding-registers view binds to,
 * starting at 0 and 1. Every set raises PropertyChanged, even when the value is unchanged. No
 * range check is done here; the view's input filters and button checks bound the values before
 * they are converted to ushort.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    public class ReadHoldingRegistersViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private int startAddress;
        private int registerCount;

        public int StartAddress
        {
            get => startAddress;
            set
            {
                startAddress = value;
                NotifyPropertyChanged(nameof(StartAddress));
            }
        }


        public ReadHoldingRegistersViewModel()
        {
            StartAddress = 0;
            RegisterCount = 1;
        }

        public int RegisterCount
        {
            get => registerCount;
            set
            {
                registerCount = value;
                NotifyPropertyChanged(nameof(RegisterCount));
            }
        }
    }
}
