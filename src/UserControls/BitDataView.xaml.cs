/*
 * Shows one coil or discrete input bound to a BitRegisterDataHolder. The label text depends on the
 * bit type. In a slave window, a double-click flips the bit's value.
 */
using Serial_Wizard.DataClasses;
using System.Windows;
using System.Windows.Input;

namespace Serial_Wizard.UserControls
{
    public partial class BitDataView : System.Windows.Controls.UserControl
    {
        public enum BitType
        {
            Coil,
            DiscreteInput
        }

        public BitRegisterDataHolder data;
        private readonly bool isSlaveWindow;

        public BitDataView(BitRegisterDataHolder data, bool isSlaveWindow, BitType bitType)
        {
            InitializeComponent();
            // Setting DataContext to the holder lets the XAML bindings show and follow its values.
            DataContext = data;
            this.data = data;
            this.isSlaveWindow = isSlaveWindow;

            switch (bitType)
            {
                case BitType.Coil:
                    bitTypeLabel.Text = "Coil ";
                    break;
                case BitType.DiscreteInput:
                    bitTypeLabel.Text = "Input ";
                    break;
                default:
                    break;
            }
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only slave windows toggle on double-click; in other windows the view is
            // display-only.
            if (!isSlaveWindow) return;

            if (sender is BitDataView userControl)
            {
                // Any value other than 1 becomes 1, and 1 becomes 0.
                userControl.data.CoilValue = userControl.data.CoilValue == 1 ? 0 : 1;
            }
        }
    }
}
