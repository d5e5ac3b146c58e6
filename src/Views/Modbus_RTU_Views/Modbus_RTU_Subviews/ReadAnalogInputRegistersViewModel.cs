/*
 * Holds the start address and register count for the input-register window, raising
 * PropertyChanged on each assignment so bound controls refresh. A new instance asks for one
 * register at address 0.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    public class ReadAnalogInputRegistersViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The setters pass their names explicitly, so the CallerMemberName default is not relied
        /// on.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int startAddress;
        public int StartAddress
        {
            get { return startAddress; }
            set
            {
                // There is no equality check, so setting the same value still notifies.
                startAddress = value;
                this.NotifyPropertyChanged("StartAddress");
            }
        }

        public ReadAnalogInputRegistersViewModel()
        {
            this.StartAddress = 0;
            this.RegisterCount = 1;
        }

        private int registerCount;
        public int RegisterCount
        {
            get { return registerCount; }
            set
            {
                registerCount = value;
                this.NotifyPropertyChanged("RegisterCount");
            }
        }
    }
}
