/*
 * Holds one coil's number, address and on/off value for data binding, and turns the value into an
 * LED brush so a view can colour an indicator from CoilValue alone. Every property setter raises
 * PropertyChanged under its own name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Serial_Wizard.DataClasses
{
    public class BitRegisterDataHolder : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private int coilNumber;
        public int CoilNumber
        {
            get { return coilNumber; }
            set
            {
                this.coilNumber = value;
                NotifyPropertyChanged();
            }
        }

        private int dataAddress;
        public int DataAddress
        {
            get { return dataAddress; }
            set
            {
                this.dataAddress = value;
                NotifyPropertyChanged();
            }
        }

        private int coilValue;
        public int CoilValue
        {
            get { return coilValue; }
            set
            {
                this.coilValue = value;
                // A value of 1 gives lime green and any other value, 0 included, gives red;
                // because the LedFillColor setter notifies too, one CoilValue assignment raises
                // LedFillColor first and then CoilValue.
                LedFillColor = (coilValue == 1) ? new SolidColorBrush(Colors.LimeGreen) : new SolidColorBrush(Colors.Red);
                NotifyPropertyChanged();
            }
        }

        private SolidColorBrush ledFillColor;

        public SolidColorBrush LedFillColor
        {
            get { return ledFillColor; }
            set
            {
                ledFillColor = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Starts red so the LED matches the default coilValue of 0 before any value is set.
        /// </summary>
        public BitRegisterDataHolder() {
            LedFillColor = new SolidColorBrush(Colors.Red);
        }
    }
}
