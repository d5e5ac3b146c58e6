/*
 * Collects an input register start address and register count, checks them and delivers them to
 * subscribers of configureInputRegistersEventHandler. The two boxes are registered with
 * ConfigurationRange.Wire when constructed, screened keystroke by keystroke with
 * ConfigurationRange.Preview, and checked with ConfigurationRange.Validate before OkButton_Click
 * runs its own empty-field checks. After a confirmed count, the values are parsed into
 * ConfigureInputRegistersEventArgs, the event fires and the window hides; Cancel and close
 * requests hide it too.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Serial_Wizard.Views.Modbus_RTU_Views.Modbus_RTU_Subviews
{
    /// <summary>
    /// Interaction logic for ConfigureInputRegistersView.xaml
    /// </summary>
    public partial class ConfigureInputRegistersView : Window
    {
        public delegate void ConfigureInputRegistersEventHandler(object sender, ConfigureInputRegistersEventArgs e);

        /// <summary>
        /// Fires from OkButton_Click only, after all checks pass; the null-conditional Invoke makes
        /// an unsubscribed event a no-op.
        /// </summary>
        public event ConfigureInputRegistersEventHandler? configureInputRegistersEventHandler;
        public ConfigureInputRegistersView()
        {
            InitializeComponent();
            ConfigurationRange.Wire(RegisterStartAddressTextBox, registerCountTextBox);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window object alive for later Show calls, while Hide
            // gives the user the effect of closing.
            e.Cancel = true;
            Hide();
        }


        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, which is when this handler
            // runs.
            DragMove();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Validate gets the start address box first and the count box second, the order used
            // for Wire in the constructor.
            if (!ConfigurationRange.Validate(RegisterStartAddressTextBox, registerCountTextBox)) return;

            var status = false;
            // An empty count box is marked with WorkspaceDanger at thickness 2, and status lets
            // the start address check still run.
            if (registerCountTextBox.Text == "")
            {
                registerCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceDanger");
                registerCountTextBox.BorderThickness = new System.Windows.Thickness(2);
                status = true;
            }
            else
            {
                registerCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
                registerCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            }
            if (RegisterStartAddressTextBox.Text == "")
            {
                RegisterStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceDanger");
                RegisterStartAddressTextBox.BorderThickness = new System.Windows.Thickness(2);
                status = true;
            }
            else
            {
                RegisterStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
                RegisterStartAddressTextBox.BorderThickness = new System.Windows.Thickness(1);
            }

            // Any empty box stops the click here, after both have been marked.
            if (status == true) return;

            registerCountTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            RegisterStartAddressTextBox.BorderBrush = (System.Windows.Media.Brush)FindResource("WorkspaceLine");
            RegisterStartAddressTextBox.BorderThickness = new System.Windows.Thickness(1);
            registerCountTextBox.BorderThickness = new System.Windows.Thickness(1);

            // Both boxes are non-empty here, which int.Parse needs; text outside Int32 range would
            // still make it throw.
            var registerCount = int.Parse(registerCountTextBox.Text);
            // The threshold is exclusive: 500 goes through, 501 asks first, and No leaves the
            // dialog open without raising the event.
            if (registerCount > 500)
            {
                if (WorkspaceMessageBox.Show(this, "The number of registers exceeds 500. Depending on your system's performance, this process may take some time and the software might freeze for a while. Insufficient memory could cause your system to crash. Do you wish to continue?", "Warning !!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) return;
            }
            var registerStartAddress = int.Parse(RegisterStartAddressTextBox.Text);
            configureInputRegistersEventHandler?.Invoke(this, new ConfigureInputRegistersEventArgs(registerCount, registerStartAddress));
            Hide();

        }

        private void RegisterStartAddressTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ConfigurationRange.Preview(sender, e, count: false);
        }

        private bool IsMatch(string input)
        {
            // Whole-string single-digit match: "9" is true, while "99" and "" are false.
            return Regex.IsMatch(input, "^[0-9]$");
        }

        private void registerCountTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ConfigurationRange.Preview(sender, e, count: true);
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }


    /// <summary>
    /// The first argument is the register count and the second is the start address.
    /// </summary>
    public class ConfigureInputRegistersEventArgs
    {
        public int RegisterCount;
        public int RegisterStartAddress;
        /// <summary>
        /// The constructor keeps the summary's order, count then start address, which
        /// OkButton_Click follows when it builds the args.
        /// </summary>
        public ConfigureInputRegistersEventArgs(int registerCount, int registerStartAddress)
        {
            RegisterCount = registerCount;
            RegisterStartAddress = registerStartAddress;
        }
    }
}
