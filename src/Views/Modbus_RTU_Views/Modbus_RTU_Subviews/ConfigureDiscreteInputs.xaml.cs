/*
 * Collects a discrete input start address and count, checks them and passes them to subscribers of
 * ConfigureDiscreteInputssEvent as ConfigureDiscreteOutputCoilsEventArgs. ConfigurationRange.Wire
 * links the two boxes at construction, ConfigurationRange.Preview screens each keystroke, and
 * ConfigurationRange.Validate runs first when OK is pressed. Cancel and the window's own close
 * both hide it, so one instance can be shown repeatedly.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for ConfigureDiscreteInputs.xaml
    /// </summary>
    public partial class ConfigureDiscreteInputs : Window
    {
        public delegate void ConfigureDiscreteInputsEventHandler(object sender, ConfigureDiscreteOutputCoilsEventArgs e);
        public event ConfigureDiscreteInputsEventHandler? ConfigureDiscreteInputssEvent;
        public ConfigureDiscreteInputs()
        {
            InitializeComponent();
            // The boxes are passed start address first and count second, the same order Validate
            // receives them in OkButton_Click.
            ConfigurationRange.Wire(CoilStartAddressTextBox, coilCountTextBox);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be held, which this handler guarantees.
            DragMove();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // If Validate fails, the method stops before any of its own border changes, parsing or
            // event.
            if (!ConfigurationRange.Validate(CoilStartAddressTextBox, coilCountTextBox)) return;

            var status = false;
            // Both boxes are examined before status is acted on, so two empty boxes are both
            // marked with the WorkspaceDanger brush at thickness 2.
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

            coilCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            CoilStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            CoilStartAddressTextBox.BorderThickness = new System.Windows.Thickness(1);
            coilCountTextBox.BorderThickness = new System.Windows.Thickness(1);

            // Text here is non-empty and has passed Validate; int.Parse still throws on text that
            // is not an integer within Int32 range.
            var coilCount = int.Parse(coilCountTextBox.Text);
            // Example: 500 skips the prompt and 501 raises it; answering No keeps the dialog open
            // with its values.
            if (coilCount > 500)
            {
                if (WorkspaceMessageBox.Show(this, "The number of discrete inputs exceeds 500. Depending on your system's performance, this process may take some time and the software might freeze for a while. Insufficient memory could cause your system to crash. Do you wish to continue?", "Warning !!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) return;
            }
            var coilStartAddress = int.Parse(CoilStartAddressTextBox.Text);
            ConfigureDiscreteInputssEvent?.Invoke(this, new ConfigureDiscreteOutputCoilsEventArgs(coilCount, coilStartAddress));
            Hide();
        }

        private void CoilCountTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ConfigurationRange.Preview(sender, e, count: true);
        }

        private bool IsMatch(string input)
        {
            // Anchored single-digit test: "5" passes, while "55" and "x" fail.
            return Regex.IsMatch(input, "^[0-9]$");
        }


        private void CoilStartAddressTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ConfigurationRange.Preview(sender, e, count: false);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the window object reusable, matching
            // what Cancel and OK do.
            e.Cancel = true;
            Hide();
        }
    }


    /// <summary>
    /// Two public fields set once by the constructor; the count comes before the start address, as
    /// OkButton_Click passes them.
    /// </summary>
    public class ConfigureDiscreteOutputCoilsEventArgs
    {
        public int CoilCount;
        public int CoilStartAddress;
        public ConfigureDiscreteOutputCoilsEventArgs(int coilCount, int coilStartAddress)
        {
            CoilCount = coilCount;
            CoilStartAddress = coilStartAddress;
        }
    }
}
