using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// View model for the discrete-input request form. Both properties raise change notifications
    /// so the bound text boxes follow code-side changes.
    /// </summary>
    public class ReadDiscreteInputsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the property name when none is passed; the setters here pass
        /// it explicitly anyway.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private int startAddress;
        private int coilCount;

        public int StartAddress
        {
            get => startAddress;
            set
            {
                startAddress = value;
                NotifyPropertyChanged(nameof(StartAddress));
            }
        }


        /// <summary>
        /// Defaults go through the property setters, so any bound view sees a start address of 0
        /// and a count of 1 as soon as it binds.
        /// </summary>
        public ReadDiscreteInputsViewModel()
        {
            StartAddress = 0;
            CoilCount = 1;
        }

        public int CoilCount
        {
            get => coilCount;
            set
            {
                coilCount = value;
                NotifyPropertyChanged(nameof(CoilCount));
            }
        }
    }
}
