/*
 * View model for the discrete-inputs window. StartAddress starts at 0, and CoilCount, which holds
 * the input count, starts at 1; each setter raises PropertyChanged with the property's name.
 */
using System.ComponentModel;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    public class ReadDiscreteInputsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// There is no CallerMemberName here, so each caller must pass the property name, as both
        /// setters do.
        /// </summary>
        void NotifyPropertyChanged(string propertyName = "")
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
                startAddress = value;
                this.NotifyPropertyChanged("StartAddress");
            }
        }


        public ReadDiscreteInputsViewModel()
        {
            this.StartAddress = 0;
            this.CoilCount = 1;
        }

        private int coilCount;
        public int CoilCount
        {
            get { return coilCount; }
            set
            {
                coilCount = value;
                this.NotifyPropertyChanged("CoilCount");
            }
        }
    }
}
