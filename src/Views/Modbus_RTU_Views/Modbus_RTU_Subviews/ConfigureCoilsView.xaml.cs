/*
 * Collects a coil start address and a coil count, checks them and hands them to subscribers of
 * ConfigureCoilsEvent. Both text boxes are registered with ConfigurationRange.Wire, screened per
 * keystroke by ConfigurationRange.Preview and checked by ConfigurationRange.Validate when OK is
 * pressed. OkButton_Click then flags empty boxes, asks for confirmation above 500 coils, parses
 * both values, raises the event and hides the window.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for ConfigureCoilsView.xaml
    /// </summary>
    public partial class ConfigureCoilsView : Window
    {
        public delegate void ConfigureCoilsEventHandler(object sender, ConfigureCoilsEventArgs e);
        public event ConfigureCoilsEventHandler? ConfigureCoilsEvent;

        public ConfigureCoilsView()
        {
            InitializeComponent();
            ConfigurationRange.Wire(CoilStartAddressTextBox, coilCountTextBox);
        }


        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CoilStartAddressTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The count flag tells the shared Preview which box is being typed in: false for the
            // start address, true for the count.
            ConfigurationRange.Preview(sender, e, count: false);
        }

        private void CoilCountTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ConfigurationRange.Preview(sender, e, count: true);
        }

       
        private bool IsMatch(string input)
        {
            // True only for one digit character: "7" matches, while "12" and "a" do not, because
            // of the ^ and $ anchors.
            return Regex.IsMatch(input, "^[0-9]$");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps this instance and its typed text, so the caller can show it again.
            Hide();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ConfigurationRange.Validate(CoilStartAddressTextBox, coilCountTextBox)) return;

            // status collects every empty box rather than returning at the first, so both boxes
            // can be highlighted in one click.
            var status = false;
            if (coilCountTextBox.Text == "")
            {
                coilCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceDanger");
                coilCountTextBox.BorderThickness = new System.Windows.Thickness(2);
                status = true;
            }
            else
            {
                coilCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
                CoilStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            }
            if (CoilStartAddressTextBox.Text == "")
            {
                CoilStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceDanger");
                CoilStartAddressTextBox.BorderThickness = new System.Windows.Thickness(2);
                status = true;
            }
            else
            {
                CoilStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
                CoilStartAddressTextBox.BorderThickness = new System.Windows.Thickness(1);
            }

            if (status == true) return;

            // Reached only with both boxes filled, so this resets any WorkspaceDanger highlight
            // left by an earlier click.
            coilCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            CoilStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            CoilStartAddressTextBox.BorderThickness = new System.Windows.Thickness(1);
            coilCountTextBox.BorderThickness = new System.Windows.Thickness(1);

            var coilCount = int.Parse(coilCountTextBox.Text);
            // Strictly greater: 500 goes straight through, 501 shows the Yes/No warning, and No
            // returns with the window still open and no event raised.
            if (coilCount > 500)
            {
                if (WorkspaceMessageBox.Show(this, "The number of coils exceeds 500. Depending on your system's performance, this process may take some time and the software might freeze for a while. Insufficient memory could cause your system to crash. Do you wish to continue?", "Warning !!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) return;
            }
            var coilStartAddress = int.Parse(CoilStartAddressTextBox.Text);
            // With no subscriber ?.Invoke does nothing and the window still hides; the args take
            // the count before the start address.
            ConfigureCoilsEvent?.Invoke(this, new ConfigureCoilsEventArgs(coilCount, coilStartAddress));
            Hide();
        }
    }

    public class ConfigureCoilsEventArgs
    {
        public int CoilCount;
        public int CoilStartAddress;
        public ConfigureCoilsEventArgs(int coilCount, int coilStartAddress)
        {
            CoilCount = coilCount;
            CoilStartAddress = coilStartAddress;
        }
    }
}
