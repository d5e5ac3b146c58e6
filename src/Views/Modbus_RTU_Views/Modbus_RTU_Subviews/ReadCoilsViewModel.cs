/*
 * The coil-read view model is nested inside ReadCoilsView and holds StartAddress and CoilCount for
 * data binding. Each set raises PropertyChanged with the property's name. The constructor sets 0
 * and 1, so a fresh window asks for one coil at address 0.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    public partial class ReadCoilsView : Window
    {
        public class ReadCoilsViewModel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler? PropertyChanged;

            /// <summary>
            /// CallerMemberName would supply the caller's name, but the setters pass theirs
            /// explicitly.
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
                    // Repeated identical assignments still raise the event, because there is no
                    // equality check.
                    startAddress = value;
                    this.NotifyPropertyChanged("StartAddress");
                }
            }

            public ReadCoilsViewModel()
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
                    // CoilCount feeds the count field of the request frame through
                    // Convert.ToUInt16 in the view's click handlers.
                    coilCount = value;
                    this.NotifyPropertyChanged("CoilCount");
                }
            }
        }
    }
}
